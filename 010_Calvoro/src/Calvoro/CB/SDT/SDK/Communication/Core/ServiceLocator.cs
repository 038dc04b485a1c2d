/*
 * Creates and caches one Service per concrete type for a tab page. The first request builds the
 * service by reflection, initializes it with a data accessor made by the DataAccessor controller
 * for that type and page, and stores it. Later requests reuse the cached instance after resetting
 * its context to null. Each request raises ServiceRequested, and Dispose disposes every cached
 * service and blocks further requests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Calvoro.CB.SDT.SDK.Communication.Xml;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public class ServiceLocator : IServiceLocator, IDisposable
    {
        SDTBaseTabPage _baseTabPage;
        XmlRegistersList _xmlRegistersList;
        Dictionary<Type, Service> _allocatedServices;
        bool _disposing;

        internal event Action<Type, Service> ServiceRequested;

        internal ServiceLocator(SDTBaseTabPage baseTabPage, XmlRegistersList xmlRegistersList)
        {
            _baseTabPage = baseTabPage;
            _xmlRegistersList = xmlRegistersList;
            _allocatedServices = new Dictionary<Type, Service>();
            _disposing = false;
        }

        public T GetService<T>() where T : Service
        {
            if (_disposing)
                throw new ObjectDisposedException(ToString());

            var type = typeof(T);

            // Allocate/initialize the service if it does not exist yet
            if (!_allocatedServices.ContainsKey(type))
            {
                // Needs a public parameterless constructor; the service is cached only after
                // Initialize succeeds.
                var service = Activator.CreateInstance<T>();

                service.Initialize(this, DataAccessor.Controller.GetInstance().CreateDataAccessor(type, _baseTabPage), _xmlRegistersList);
                _allocatedServices.Add(type, service);
            }
            else
                _allocatedServices[type].SetContext(null);

            _raiseServiceRequestedEvent(type);

            // Return the type-cast service
            return (T)_allocatedServices[type];
        }

        public Service GetService(Type type)
        {
            if (_disposing)
                throw new ObjectDisposedException(ToString());

            // IsSubclassOf is false for Service itself, so only derived types pass.
            if (!type.IsSubclassOf(typeof(Service)))
                throw new ArgumentException("type has to inherit the Service class");

            // Allocate/initialize the service if it does not exist yet
            if (!_allocatedServices.ContainsKey(type))
            {
                var service = (Service)Activator.CreateInstance(type);

                service.Initialize(this, DataAccessor.Controller.GetInstance().CreateDataAccessor(type, _baseTabPage), _xmlRegistersList);
                _allocatedServices.Add(type, service);
            }
            else
                _allocatedServices[type].SetContext(null);

            _raiseServiceRequestedEvent(type);

            return _allocatedServices[type];
        }

        void _raiseServiceRequestedEvent(Type type)
        {
            if (ServiceRequested != null)
            {
                // Frame 2 skips this method and GetService, so the event reports the type whose
                // method called GetService.
                var stackFrame = new StackFrame(2);
                var menthodBase = stackFrame.GetMethod();
                var declaringType = menthodBase.DeclaringType;
                ServiceRequested(declaringType, _allocatedServices[type]);
            }
        }

        public void Dispose()
        {
            // Set first, so any later GetService call throws ObjectDisposedException.
            _disposing = true;

            foreach (var service in _allocatedServices)
                service.Value.Dispose();

            _allocatedServices.Clear();
        }
    }
}
