/*
 * Hands out one Service per requested type. Each service is created and initialized on the first
 * request with this locator, the tab page and the register list, and reused afterwards. Requests
 * throw once the locator is disposed or while IsAccessEnabled is false. Dispose stops and disposes
 * every cached service.
 */
using Calvoro.CB.SDT.SDK.Logging;
using System;
using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public class DirectAccessServiceLocator : IServiceLocator, IDisposable
    {
        private SDTBaseTabPage _baseTabPage;
        private Xml.XmlRegistersList _xmlRegistersList;
        private Dictionary<Type, Service> _allocatedServices;
        /// <summary>
        /// Set at the start of Dispose and never reset.
        /// </summary>
        private bool _disposing;
        public bool IsDisposed
        {
            get
            {
                return _disposing;
            }
        }

        /// <summary>
        /// Defaults to false, so GetService throws until this is set.
        /// </summary>
        internal bool IsAccessEnabled { get; set; }

        internal DirectAccessServiceLocator(SDTBaseTabPage baseTabPage, Xml.XmlRegistersList xmlRegistersList)
        {
            _baseTabPage = baseTabPage;
            _xmlRegistersList = xmlRegistersList;
            _allocatedServices = new Dictionary<Type, Service>();
            _disposing = false;
        }

        public T GetService<T>() where T : Service
        {
            if (_disposing)
            {
                throw new ObjectDisposedException(ToString());
            }
            if (!IsAccessEnabled)
            {
                throw new Exception("Direct access is disabled");
            }

            Type serviceType = typeof(T);

            // Keyed by the requested T, and Activator.CreateInstance<T> needs a public
            // parameterless constructor.
            if (!_allocatedServices.ContainsKey(serviceType))
            {
                T service = Activator.CreateInstance<T>();
                service.Initialize(this, _baseTabPage, _xmlRegistersList);
                _allocatedServices.Add(serviceType, service);
                System.Diagnostics.Trace.WriteLine($"Add service type {serviceType} service {service.GetType().FullName}");
            }
            else
            {
                // A reused service has its context reset to null before it is returned; a newly
                // created one does not get SetContext called.
                _allocatedServices[serviceType].SetContext(null);
            }

            return (T)_allocatedServices[serviceType];
        }

        public void Dispose()
        {
            SDTLogger.Debug("Dispose DirectAccessServiceLocator");

            // Set before the services are stopped, so any GetService call made during teardown
            // throws ObjectDisposedException.
            _disposing = true;
            if (_allocatedServices != null)
            {
                foreach (KeyValuePair<Type, Service> kvp in _allocatedServices)
                {
                    // Each service is stopped before it is disposed.
                    kvp.Value.Stop();
                    kvp.Value.Dispose();
                }
                _allocatedServices.Clear();
            }
        }
    }
}
