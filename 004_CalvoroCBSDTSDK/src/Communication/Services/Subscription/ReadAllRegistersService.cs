/*
 * Wraps a private SubscriptionService so that every register whose protocol is ExtendedOpenbus can
 * be read in one one-shot request. OnInitialized builds the list of register names and initializes
 * the inner service. Start, stop, pause, resume and dispose each run the base step first and then
 * pass the call to the inner service. Saving and restoring context only wraps and unwraps the
 * inner service's context. RequestAllRegistersAsync depends on OnInitialized having run, because
 * _allRegisters is set only there.
 */
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    /// <summary>
    /// Saved state for ReadAllRegistersService, which holds nothing but the inner subscription
    /// service's context.
    /// </summary>
    internal class ReadAllRegistersServiceContext : IServiceContext
    {
        public Type ServiceType => typeof(ReadAllRegistersService);

        public IServiceContext _subscriptionServiceContext;
    }

    /// <summary>
    /// Reads all Extended Openbus registers from the device in a single request
    /// </summary>
    public class ReadAllRegistersService : Service
    {
        /// <summary>
        /// A single-member enum that serves as both the update type and the data type of the inner
        /// service.
        /// </summary>
        internal enum Request { AllRegisters }

        private readonly SubscriptionService<Request, Request> _subscriptionService;

        private XmlRegistersList _xmlRegistersList;

        /// <summary>
        /// Null until OnInitialized fills it with the names of the ExtendedOpenbus registers.
        /// </summary>
        private string[] _allRegisters;


        public ReadAllRegistersService() : base()
        {
            _subscriptionService = new SubscriptionService<Request, Request>();
        }


        protected override IServiceContext OnGetContext()
        {
            return new ReadAllRegistersServiceContext()
            {
                _subscriptionServiceContext = _subscriptionService.GetContext(),
            };
        }

        public void RequestAllRegistersAsync(Action<Dictionary<string, object>> dataReady)
        {
            // One request of Single priority in OneShot mode; the lambda drops the request-type
            // argument and passes only the values dictionary to the caller.
            _subscriptionService.RequestRegistersAsync(Request.AllRegisters, _allRegisters, RequestPriority.Single, SDTSubscriptionMode.OneShot, (t, values) => _allDataReady(dataReady, values));
        }

        void _allDataReady(Action<Dictionary<string, object>> dataReady, Dictionary<string, object> values)
        {
            dataReady.Invoke(values);
        }

        /// <summary>
        /// Очистка списка запросов и прерывание неспшного opсycle
        /// </summary>
        public void CancelRequest()
        {
            //cancel continios openCycle
            _subscriptionService.BreakReadData();

            //Remove request
            _subscriptionService.RemoveAllRequests();
        }


        protected override void OnSetContext(IServiceContext context)
        {
            // The cast throws if the context was produced by a different service type.
            _subscriptionService.SetContext(((ReadAllRegistersServiceContext)context)._subscriptionServiceContext);
        }

        protected override void OnSetNullContext()
        {
            _subscriptionService.SetContext(null);
        }

        protected override void OnInitialized(IServiceLocator serviceLocator, IDataProvider dataProvider, XmlRegistersList xmlRegistersList)
        {
            _xmlRegistersList = xmlRegistersList;
            // Keeps the keys (register names) whose protocol value is ExtendedOpenbus, in the
            // registers list's enumeration order.
            _allRegisters = _xmlRegistersList.RegistersList.Where(i => i.Value == RegisterProtocol.ExtendedOpenbus).Select(i => i.Key).ToArray();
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
            Trace.WriteLine("ReadAllRegisters paused");
            base.OnPaused();
            _subscriptionService.Pause();
        }
        protected override void OnResumed()
        {
            Trace.WriteLine("ReadAllRegisters resumed");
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
