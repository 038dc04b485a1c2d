/*
 * Creates and caches one Service per concrete type for a tab page. A first request instantiates
 * the type, initializes it with a data accessor from DataAccessor.Controller and the shared
 * register list, and stores it. Later requests return the same instance after resetting its
 * context with SetContext(null). Every request raises ServiceRequested. Dispose disposes each
 * cached service and makes further requests throw.
 */
using Calvoro.CB.SDT.SDK.Communication.Xml;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public class ServiceLocator : IServiceLocator, IDisposable
    {
        private SDTBaseTabPage _baseTabPage;
        private XmlRegistersList _xmlRegistersList;
        private Dictionary<Type, Service> _allocatedServices;
        private bool _disposing;

        /// <summary>
        /// Arguments are the type declaring the method that called GetService, and the returned
        /// service.
        /// </summary>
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
            {
                throw new ObjectDisposedException(this.ToString());
            }

            Type type = typeof(T);

            // Initialize runs before Add, so if it throws, the type is not cached and the next
            // request tries again.
            if (!_allocatedServices.ContainsKey(type))
            {
                T service = Activator.CreateInstance<T>();
                service.Initialize(this, (IDataProvider)DataAccessor.Controller.GetInstance().CreateDataAccessor(type, _baseTabPage), _xmlRegistersList);
                _allocatedServices.Add(type, service);
            }
            else
            {
                _allocatedServices[type].SetContext(null);
            }

            _raiseServiceRequestedEvent(type);

            return (T)_allocatedServices[type];
        }

        public Service GetService(Type type)
        {
            if (_disposing)
            {
                throw new ObjectDisposedException(this.ToString());
            }

            // IsSubclassOf is false for Service itself, so only derived types pass.
            if (!type.IsSubclassOf(typeof(Service)))
            {
                throw new ArgumentException("type has to inherit the Service class");
            }

            if (!_allocatedServices.ContainsKey(type))
            {
                Service service = (Service)Activator.CreateInstance(type);
                service.Initialize(this, (IDataProvider)DataAccessor.Controller.GetInstance().CreateDataAccessor(type, _baseTabPage), _xmlRegistersList);
                _allocatedServices.Add(type, service);
            }
            else
            {
                _allocatedServices[type].SetContext(null);
            }

            _raiseServiceRequestedEvent(type);

            return _allocatedServices[type];
        }

        private void _raiseServiceRequestedEvent(Type type)
        {
            if (ServiceRequested != null)
            {
                // Frame 0 is this method and frame 1 is GetService, so frame 2 is the code that
                // asked for the service.
                var stackFrame = new StackFrame(2).GetMethod().DeclaringType;
                ServiceRequested(stackFrame, _allocatedServices[type]);
            }
        }
        
        /// <summary>
        /// The flag is set first, so any GetService call from here on throws
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            _disposing = true;

            foreach (KeyValuePair<Type, Service> service in _allocatedServices)
            {
                service.Value.Dispose();
            }
            _allocatedServices.Clear();
        }
    }
}
