/*
 * Builds one view and one presenter for each registered view type, keeps them for its lifetime,
 * and switches which presenter is active. The service locator reports service requests, and these
 * are recorded under each presenter type. Those lists drive pausing, saving and restoring service
 * contexts when the active presenter changes. They also drive pausing when the connection drops
 * and resuming when vital signs arrive. Initialize has to run before ActivateView, because only
 * allocated views can be activated. Dispose unhooks the static connection event handlers
 * subscribed in the constructor.
 */
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Calvoro.CBIB.Public;
using Calvoro.CBIB.Public.Data;
using Calvoro.CB.SDT.SDK.Logging;

namespace Calvoro.CB.SDT.SDK.MVP
{
    internal class MVPManager : IDisposable
    {
        private readonly ServiceLocator _serviceLocator;
        private DialogService _dialogService;
        /// <summary>
        /// Starts as Sleep, so only a later change away from Connected pauses services, not the
        /// first reported state.
        /// </summary>
        private OpenbusConnectionStatus _lastConnectionState;

        /// <summary>
        /// Maps each allocated view type to its presenter type; ActivateView throws for any view
        /// whose type is missing here.
        /// </summary>
        private readonly Dictionary<Type, Type> _viewPresenterPairs;
        /// <summary>
        /// One presenter instance per presenter type, reused across activations, so its initialized
        /// flag and saved context persist between switches.
        /// </summary>
        private readonly Dictionary<Type, PresenterContextContainer> _presenterInstances;
        private readonly Dictionary<Type, SDTView> _viewInstances;
        /// <summary>
        /// Services each presenter type has requested from the locator, without duplicates; filled
        /// by _serviceLocator_ServiceRequested.
        /// </summary>
        private readonly Dictionary<Type, List<Service>> _presenterServices;
        /// <summary>
        /// Optional per-view predicates deciding whether the view appears in the button bar; views
        /// that have one start hidden.
        /// </summary>
        private readonly Dictionary<Type, Func<DirectAccessServiceLocator, bool>> _viewIsVisibleConditions;

        public MVPManager(ServiceLocator serviceLocator, DialogService dialogService)
        {
            _serviceLocator = serviceLocator;
            _lastConnectionState = OpenbusConnectionStatus.Sleep;
            this._dialogService = dialogService;

            _viewPresenterPairs = new Dictionary<Type, Type>();
            _presenterInstances = new Dictionary<Type, PresenterContextContainer>();
            _viewInstances = new Dictionary<Type, SDTView>();
            _presenterServices = new Dictionary<Type, List<Service>>();
            _viewIsVisibleConditions = new Dictionary<Type, Func<DirectAccessServiceLocator, bool>>();

            // Subscribing here lets services requested later be recorded under the type of the
            // presenter that requested them.
            _serviceLocator.ServiceRequested += _serviceLocator_ServiceRequested;

            CalvoroAsyncConnectionInterface.OpenbusStateChanged += OnOpenBusStateChanged;
            CalvoroAsyncConnectionInterface.VitalSignsReceived += OnVitalsReady;
        }

        /// <summary>
        /// Restarts the active presenter's services once vital signs arrive; OnActivated is
        /// repeated only when that presenter's IsActive flag is false.
        /// </summary>
        private void OnVitalsReady()
        {
            //Reactivate services
            _activateAndResumeServices();
            if(ActivePresenter != null && ActivePresenter.IsActive == false)
            {
                ActivePresenter?.OnActivated();
            }
        }

        /// <summary>
        /// Pauses only on a transition out of Connected: Connected followed by Sleep pauses once,
        /// while a second Sleep does nothing because the last state is no longer Connected.
        /// </summary>
        private void OnOpenBusStateChanged(OpenbusConnectionInfo info)
        {
            // Trigger Services on Standby, when comming from connected state
            if (info.State != OpenbusConnectionStatus.Connected && _lastConnectionState == OpenbusConnectionStatus.Connected)
            {
                _deactivateAndPauseServices();
            }

            _lastConnectionState = info.State;
        }

        public PresenterContextContainer ActivePresenter { get; private set; }

        /// <summary>
        /// Adds every visibility condition from each configuration, but allocates a view-presenter
        /// pair only when some tab's ClassName equals the view type's full name; a key repeated
        /// across configurations makes Dictionary.Add throw.
        /// </summary>
        public void Initialize(Configuration[] configuration, XmlTabCollection xmlconfiguration)
        {
            foreach (Configuration config in configuration)
            {
                foreach (KeyValuePair<Type, Func<DirectAccessServiceLocator, bool>> visibilityCondition in config.ViewIsVisibleConditions)
                    _viewIsVisibleConditions.Add(visibilityCondition.Key, visibilityCondition.Value);

                foreach (KeyValuePair<Type, Type> viewPresenter in config.ViewPresenterDictionary)
                {
                    if(xmlconfiguration.Tabs.Any(tab => tab.ClassName == viewPresenter.Key.ToString()))
                        AllocateViewPresenter(viewPresenter.Key, viewPresenter.Value);
                }
            }
        }

        /// <summary>
        /// Execute each stored condition in _viewIsVisibleConditions and sets IsVibleInButtonBar to corresponding view (if view instance exists)
        /// </summary>
        public void ExecuteViewIsVisibleConditions(DirectAccessServiceLocator directServiceLocator)
        {
            foreach (KeyValuePair<Type, Func<DirectAccessServiceLocator, bool>> condition in _viewIsVisibleConditions)
            {
                // Conditions for views that were never allocated are skipped; a condition that
                // throws is logged, leaves that view's flag unchanged, and the loop moves on to
                // the next.
                try
                {
                    if (_viewInstances.ContainsKey(condition.Key))
                        _viewInstances[condition.Key].SetIsVisibleInButtonBar(condition.Value(directServiceLocator));
                }
                catch (Exception e)
                {
                    SDTLogger.Debug("View IsVisible Condition Exception:", e);
                }
            }
        }

        public IEnumerable<SDTView> GetViews()
        {
            // ToArray returns a snapshot, so callers never iterate the live dictionary.
            return _viewInstances.Select(i => i.Value).ToArray();
        }

        /// <summary>
        /// Order matters. The outgoing presenter's services are paused and their contexts saved
        /// before it is told it is deactivated. The incoming presenter is then initialized once,
        /// gets its saved contexts back and has its services resumed, and only then receives
        /// OnActivated. Activating the view that is already active runs the same cycle on the same
        /// presenter.
        /// </summary>
        public void ActivateView(SDTView view)
        {
            Type viewType = view.GetType();
            if(_viewPresenterPairs.ContainsKey(viewType) == false)
                throw new Exception(string.Format("View:{0} is not registered", viewType));

            //Get PresentorType 
            Type presenterType = _viewPresenterPairs[viewType];

            //Update state of current active presenter
            if (ActivePresenter != null)
                ActivePresenter.IsActive = false;

            //Deactivate services related to this presenter
            _deactivateAndPauseServices();

            //Store context in active presenter
            _makeSnapshotForActivePresenterContext();

            //Inform current active presenter he's been deactivated
            if (ActivePresenter != null)
                ActivePresenter.OnDeactivated();

            ActivePresenter = _presenterInstances[presenterType];
            ActivePresenter.IsActive = true;

            // Runs only on first activation. If OnInitialized throws, the error is logged and
            // rethrown before MarkAsInitialized, so the next activation tries again. The cast
            // relies on the presenter implementing IInitializable, as Presenter<T> does.
            if (ActivePresenter.IsInitialized == false)
            {
                try
                {
                    ((IInitializable)ActivePresenter).OnInitialized(_serviceLocator, _dialogService);
                }catch(Exception ex)
                {
                    SDTLogger.Debug(string.Format("Failed to initalize Presenter:{0} Exception:{1}", presenterType, ex.ToString()));
                    throw;
                }
                
                ActivePresenter.MarkAsInitialized();
            }

            _loadContextToActivePresenter();
            _activateAndResumeServices();
            ActivePresenter.OnActivated();
        }

        /// <summary>
        /// Throws if either type is already allocated, then creates both through their
        /// parameterless constructors and injects the view into the presenter.
        /// </summary>
        public void AllocateViewPresenter(Type viewType, Type presenterType)
        {
            if(_viewInstances.ContainsKey(viewType))
                throw new Exception(string.Format("View:{0} is already allocated", viewType));

            if(_presenterInstances.ContainsKey(presenterType))
                throw new Exception(string.Format("Presenter:{0} is already allocated", presenterType));

            _viewPresenterPairs.Add(viewType, presenterType);

            SDTView viewInstance = null;
            try
            {
                viewInstance = (SDTView)Activator.CreateInstance(viewType);

                // Views governed by a condition start hidden without raising
                // IsVisibleInButtonBarChanged, until ExecuteViewIsVisibleConditions evaluates
                // them.
                if (_viewIsVisibleConditions.ContainsKey(viewType))
                    viewInstance.SetIsVisibleInButtonBarAndSkipEvent(false);
            }catch(Exception ex)
            {
                SDTLogger.Debug(string.Format("Failed to create view {0} Exception:{1}", viewType, ex.ToString()));
                throw;
            }

            PresenterContextContainer presenter = null;

            try
            {
                presenter = (PresenterContextContainer)Activator.CreateInstance(presenterType);
            }catch(Exception ex)
            {
                SDTLogger.Debug(string.Format("Failed to create presenter {0} Exception:{1}", presenterType, ex.ToString()));
                throw;
            }

            // Set through reflection because the base type has no View member; this needs a public
            // property named View, such as Presenter<T>.View, whose type accepts this view.
            PropertyInfo pi = presenter.GetType().GetProperty("View");
            pi.SetValue(presenter, viewInstance, null);

            _viewInstances.Add(viewType, viewInstance);
            _presenterInstances.Add(presenterType, presenter);
        }


        /// <summary>
        /// The locator raises this with the requesting presenter type; a service requested twice by
        /// the same presenter is listed only once.
        /// </summary>
        private void _serviceLocator_ServiceRequested(Type presenterType, Service service)
        {
            if (_presenterServices.ContainsKey(presenterType) == false)
                _presenterServices.Add(presenterType, new List<Service>());

            if (_presenterServices[presenterType].Contains(service) == false)
                _presenterServices[presenterType].Add(service);
        }

        /// <summary>
        /// Replaces the active presenter's context with contexts freshly captured from each of its
        /// services, or an empty array if it requested none, so ServiceContexts is never null after
        /// a switch.
        /// </summary>
        private void _makeSnapshotForActivePresenterContext()
        {
            //To start with no presenters instances are actived
            if (ActivePresenter == null)
                return;

            Type activePresenterType = ActivePresenter.GetType();

            //Create context
            ActivePresenter.Context = new PresenterContext();

            //Store the presenters service contexts into his context
            if(_presenterServices.ContainsKey(activePresenterType))
                ActivePresenter.Context.ServiceContexts = _presenterServices[activePresenterType].Select(s => s.GetContext()).ToArray();
            else
                ActivePresenter.Context.ServiceContexts = new IServiceContext[]{};
        }

        /// <summary>
        /// Pushes saved contexts back into services looked up by each context's ServiceType; a
        /// presenter activated for the first time has no Context and is skipped.
        /// </summary>
        private void _loadContextToActivePresenter()
        {
            if(ActivePresenter == null)
                return;

            if(ActivePresenter.Context != null)
            {
                foreach (var serviceContext in ActivePresenter.Context.ServiceContexts)
                {
                    if (serviceContext == null)
                    {
                        continue;
                    }
                    var service = _serviceLocator.GetService(serviceContext.ServiceType);
                    service.SetContext(serviceContext);
                }
            }
        }

        /// <summary>
        /// For each service of the active presenter, Pause runs before Deactivate.
        /// DeactivateAllDataAccessors runs even when the presenter requested no services.
        /// </summary>
        private void _deactivateAndPauseServices()
        {
            if (ActivePresenter == null)
                return;

            Type activePresenterType = ActivePresenter.GetType();

            //Deactivate services related to this presenter
            if (_presenterServices.ContainsKey(activePresenterType))
            {
                foreach (var service in _presenterServices[activePresenterType])
                {
                    service.Pause();
                    service.Deactivate();
                }
            }

            DataAccessor.Controller.GetInstance().DeactivateAllDataAccessors();
        }

        /// <summary>
        /// Each service is activated first. If auto start is on and the service has not started, it
        /// is started and then paused. If it resumes automatically and is paused, it is resumed.
        /// Example: auto start on, service not started, ResumeAutomatically true gives Start,
        /// Pause, Resume, and the service ends running; with ResumeAutomatically false it stays
        /// paused.
        /// </summary>
        private void _activateAndResumeServices()
        {
            if (ActivePresenter == null)
                return;

            Type activePresenterType = ActivePresenter.GetType();

            //Await activation notice from an active connection
            if (!_presenterServices.ContainsKey(activePresenterType))
                return;

            //Activate services related to this presenter
            foreach (var service in _presenterServices[activePresenterType])
            {
                service.Activate();
                //Start if not started and StartServicesAutomatically is set
                if(ActivePresenter.StartServicesAutomatically && !service.IsStarted)
                {
                    service.Start();
                    // service should only ba paused if not manual started
                    if(!service.IsPaused) service.Pause();
                }
                //Resume services
                if (service.ResumeAutomatically && service.IsPaused)
                    service.Resume();
            }
        }

        /// <summary>
        /// Unsubscribes the static connection events and the locator event first, then disposes and
        /// clears views and presenters; the pair and service maps are left untouched.
        /// </summary>
        public void Dispose()
        {
            CalvoroAsyncConnectionInterface.OpenbusStateChanged -= OnOpenBusStateChanged;
            CalvoroAsyncConnectionInterface.VitalSignsReceived -= OnVitalsReady;
            _serviceLocator.ServiceRequested -= _serviceLocator_ServiceRequested;

            foreach (KeyValuePair<Type, SDTView> entry in _viewInstances)
            {
                if (typeof(IDisposable).IsAssignableFrom(entry.Key))
                    entry.Value.Dispose();
            }

            _viewInstances.Clear();
            _viewIsVisibleConditions.Clear();

            foreach (KeyValuePair<Type, PresenterContextContainer> entry in _presenterInstances)
            {
                if (typeof(IDisposable).IsAssignableFrom(entry.Key))
                    entry.Value.Dispose();
            }

            _presenterInstances.Clear();
        }
    }
}
