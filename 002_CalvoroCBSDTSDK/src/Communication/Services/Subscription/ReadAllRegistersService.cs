/*
 * Reads every register whose protocol is ExtendedOpenbus in one one-shot pass, handing the work to
 * a private SubscriptionService keyed by the nested Request enum. OnInitialized builds the
 * register name list from the XML register list and then initializes the inner service. The start,
 * stop, pause, resume and dispose overrides call the base first and then the inner service. Saving
 * and restoring context wraps the inner service's context in ReadAllRegistersServiceContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using static Calvoro.CB.SDT.SDK.Communication.Services.Subscription.ReadAllRegistersService;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    internal class ReadAllRegistersServiceContext : IServiceContext
    {
        /// <summary>
        /// Holds the inner subscription service's context; OnGetContext fills it and OnSetContext
        /// passes it back to that service.
        /// </summary>
        public IServiceContext _subscriptionServiceContext;

        public Type ServiceType => typeof(ReadAllRegistersService);
    }

    public class ReadAllRegistersService : Service
    {
        internal enum Request
        {
            AllRegisters,
        }
        
        /// <summary>
        /// Created here rather than taken from the service locator, and disposed in Dispose.
        /// </summary>
        private readonly SubscriptionService<Request, Request> _subscriptionService;

        private XmlRegistersList _xmlRegistersList;
        
        private string[] _allRegisters;

        public ReadAllRegistersService()
        {
            _subscriptionService = new SubscriptionService<Request, Request>();
        }

        protected override IServiceContext OnGetContext()
        {
            return new ReadAllRegistersServiceContext
            {
                _subscriptionServiceContext = _subscriptionService.GetContext()
            };
        }

        /// <summary>
        /// Queues one Single-priority, one-shot request for the names collected in OnInitialized,
        /// so OnInitialized must run first. The lambda drops the update type and forwards only the
        /// name-to-value dictionary.
        /// </summary>
        public void RequestAllRegistersAsync(Action<Dictionary<string, object>> dataReady)
        {
            _subscriptionService.RequestRegistersAsync(Request.AllRegisters, _allRegisters, RequestPriority.Single, SDTSubscriptionMode.OneShot, 
            (t, values) =>
            {
                dataReady(values);
            });
        }

        public void CancelRequest()
        {
            // Breaks the read in progress before the queued requests are cleared.
            _subscriptionService.BreakReadData();
            _subscriptionService.RemoveAllRequests();
        }

        protected override void OnSetContext(IServiceContext context)
        {
            // The cast is unchecked, so a context of any other type throws InvalidCastException.
            _subscriptionService.SetContext(((ReadAllRegistersServiceContext)context)._subscriptionServiceContext);
        }


        protected override void OnSetNullContext()
        {
            _subscriptionService.SetContext(null);
        }

        protected override void OnInitialized(IServiceLocator serviceLocator, IDataProvider dataProvider, XmlRegistersList xmlRegistersList)
        {
            _xmlRegistersList = xmlRegistersList;
            // Keeps only keys mapped to ExtendedOpenbus and drops Openbus entries, so the list
            // holds names of a single protocol.
            _allRegisters = xmlRegistersList.RegistersList
                .Where(i => i.Value == RegisterProtocol.ExtendedOpenbus)
                .Select(i => i.Key).ToArray();
            
            _subscriptionService.Initialize(serviceLocator, dataProvider, xmlRegistersList);
        }
        
        protected override void OnStarted()
        {
            base.OnStarted();
            _subscriptionService.Start();
        }

        protected override void OnStopped()
        {
            base.OnStopped();
            _subscriptionService.Stop();

        }

        protected override void OnPaused()
        {
            System.Diagnostics.Trace.WriteLine("ReadAllRegisters paused");
            base.OnPaused();
            _subscriptionService.Pause();
        }

        protected override void OnResumed()
        {
            System.Diagnostics.Trace.WriteLine("ReadAllRegisters resumed");
            
            base.OnResumed();
            _subscriptionService.Resume();
        }

        public override void Dispose()
        {
            base.Dispose();
            _subscriptionService.Dispose();
        }
    }
}
