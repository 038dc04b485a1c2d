/*
 * Hands out one cached service instance per requested type, creating and initializing it on first
 * request and clearing its context to null on later ones. IsAccessEnabled must be set true before
 * GetService, which also throws once the locator is disposed. Dispose stops and disposes each
 * cached service, then empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Calvoro.CB.SDT.SDK.Communication.Xml;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
	public class DirectAccessServiceLocator : IServiceLocator, IDisposable
	{
		private SDTBaseTabPage _baseTabPage;
		private XmlRegistersList _xmlRegistersList;
		private Dictionary<Type, Service> _allocatedServices;
		/// <summary>
		/// Set only by Dispose and never reset, so a disposed locator rejects every later request.
		/// </summary>
		private bool _disposing;

		public bool IsDisposed { get { return _disposing; } }
		internal bool IsAccessEnabled { get; set; }

		internal DirectAccessServiceLocator(SDTBaseTabPage baseTabPage, XmlRegistersList xmlRegistersList)
		{
			_baseTabPage = baseTabPage;
			_xmlRegistersList = xmlRegistersList;
			_allocatedServices = new Dictionary<Type, Service>();
			_disposing = false;
		}

		public T GetService<T>() where T : Service
		{
			if (_disposing)
				throw new ObjectDisposedException(this.ToString());

			if (!this.IsAccessEnabled)
				throw new Exception("Direct access is disabled");

			Type type = typeof(T);

			// Check if the service is already allocated
			if (!_allocatedServices.ContainsKey(type)) {
				// T needs a public parameterless constructor, or this call throws.
				T service = Activator.CreateInstance<T>();
				service.Initialize(this, _baseTabPage, _xmlRegistersList);
				// Keyed by the requested type, so each type is created once.
				_allocatedServices.Add(type, service);
				Trace.WriteLine($"Add service type {type} service {service.GetType().FullName}");
			} else {
				_allocatedServices[type].SetContext(null);
			}

			return (T)_allocatedServices[type];
		}

		public void Dispose()
		{
			Logging.SDTLogger.Debug("Dispose DirectAccessServiceLocator");
			_disposing = true;

			if (_allocatedServices != null)
			{
				foreach (var entry in _allocatedServices)
				{
					entry.Value.Stop();
					entry.Value.Dispose();
				}
				_allocatedServices.Clear();
			}
		}
	}
}
