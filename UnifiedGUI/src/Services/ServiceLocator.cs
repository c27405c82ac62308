/*
 * Holds the application's single set of service instances in static fields and exposes them
 * through read-only properties. Startup calls CreatePrimaryServices to install the log and
 * SolreliaProps services, then CreateDefaultServices to install the rest and lock the locator.
 * Once _useDefaultServices is true, every setter and ClearServices throws, so the default services
 * stay fixed. Before that lock, callers may install their own implementations through the
 * individual setters and wipe them with ClearServices.
 */
using System;

namespace UnifiedGUI.Services
{
    internal static class ServiceLocator
    {
        #region Methods

        /// <summary>
        /// Must run before CreateDefaultServices, which reads the cache directory from the
        /// SolreliaProps service set here; otherwise _solreliaProps is null and that call fails.
        /// </summary>
        public static void CreatePrimaryServices(string logTitle)
        {
            // Both go through the ordinary setters, so calling this after CreateDefaultServices
            // throws.
            SetLogService(FileLogService.CreateInstance(logTitle));
            SetSolreliaPropsService(SolreliaPropsService.CreateInstance());
        }

        public static void CreateDefaultServices()
        {
            // Throwing here leaves every previously installed service untouched.
            if (_useDefaultServices)
            {
                // Can only create default services once
                throw new Exception("The services cannot be reset.");
            }

            // Most services come from their singleton Instance; TranslatorsModel and CacheService
            // are built with CreateInstance instead.
            SetDialogService(DialogService.Instance);
            SetDispatcherService(DispatcherService.Instance);
            SetGeneralService(GeneralService.Instance);
            SetProcessService(ProcessService.Instance);
            SetPropertyService(PropertyService.Instance);
            SetStatusService(StatusNotification.Instance);
            SetTranslatorsService(UnifiedGUI.CADverter.Model.TranslatorsModel.CreateInstance());
            SetViewPanelService(ViewPanelEventBroker.Instance);
            // Depends on CreatePrimaryServices having set the SolreliaProps service; the cache
            // directory comes from the "Solrelia.CacheDir" property.
            SetCacheService(CacheService.CreateInstance(_solreliaProps.GetProperty("Solrelia.CacheDir")));

            // Set last because every setter above checks this flag; setting it earlier would make
            // them throw partway through.
            _useDefaultServices = true;
        }

        /// <summary>
        /// Only usable while the defaults have not been installed, for example between setups that
        /// inject their own services. It also clears the Log and SolreliaProps slots set by
        /// CreatePrimaryServices.
        /// </summary>
        public static void ClearServices()
        {
            if (_useDefaultServices)
            {
                // Can only clear services if not default
                throw new Exception("The services cannot be cleared.");
            }

            // The slots are nulled directly rather than through the setters, and afterwards every
            // property returns null until services are set again.
            _cache = null;
            _dialog = null;
            _dispatcher = null;
            _log = null;
            _general = null;
            _process = null;
            _property = null;
            _status = null;
            _solreliaProps = null;
            _translators = null;
            _viewPanel = null;
        }

        /// <summary>
        /// Every setter follows the same pattern: it throws once the defaults are installed, and
        /// otherwise replaces the slot, overwriting any earlier value and accepting null.
        /// </summary>
        public static void SetCacheService(ICacheService cache)
        {
            if (_useDefaultServices)
            {
                throw new Exception("The Cache service cannot be overwritten");
            }

            _cache = cache;
        }

        public static void SetDialogService(IDialogService dlg)
        {
            if (_useDefaultServices)
            {
                throw new Exception("The Dialog service cannot be overwritten");
            }
            _dialog = dlg;
        }

        public static void SetDispatcherService(IDispatcher dispatcher)
        {
            if (_useDefaultServices)
            {
                throw new Exception("The Dispatcher service cannot be overwritten");
            }
            _dispatcher = dispatcher;
        }

        public static void SetLogService(ILogService log)
        {
            if (_useDefaultServices)
            {
                throw new Exception("The Log service cannot be overwritten");
            }
            _log = log;
        }

        public static void SetGeneralService(IGeneralService general)
        {
            if (_useDefaultServices)
            {
                throw new Exception("The General service cannot be overwritten");
            }
            _general = general;
        }

        public static void SetProcessService(IProcessService process)
        {
            if (_useDefaultServices)
            {
                throw new Exception("The Process service cannot be overwritten");
            }
            _process = process;
        }

        public static void SetPropertyService(IPropertyService prop)
        {
            if (_useDefaultServices)
            {
                throw new Exception("The Property service cannot be overwritten");
            }
            _property = prop;
        }

        public static void SetStatusService(IStatusService status)
        {
            if (_useDefaultServices)
            {
                throw new Exception("The Status service cannot be overwritten");
            }
            _status = status;
        }

        public static void SetSolreliaPropsService(ISolreliaProps solreliaProps)
        {
            if (_useDefaultServices)
            {
                throw new Exception("The SolreliaProps service cannot be overwritten");
            }
            _solreliaProps = solreliaProps;
        }

        public static void SetTranslatorsService(ITranslators translators)
        {
            if (_useDefaultServices)
            {
                throw new Exception("The Translators service cannot be overwritten");
            }
            _translators = translators;
        }

        public static void SetViewPanelService(IViewPanelService viewPanel)
        {
            if (_useDefaultServices)
            {
                throw new Exception("The View Panel service cannot be overwritten");
            }
            _viewPanel = viewPanel;
        }

        #endregion // Methods

        #region Fields

        /// <summary>
        /// Becomes true only in CreateDefaultServices, and nothing in this class sets it back, so
        /// the lock lasts for the life of the process.
        /// </summary>
        private static bool _useDefaultServices = false;

        private static ICacheService _cache;
        private static IDialogService _dialog;
        private static IDispatcher _dispatcher;
        private static ILogService _log;
        private static IGeneralService _general;
        private static IProcessService _process;
        private static IPropertyService _property;
        private static IStatusService _status;
        private static ISolreliaProps _solreliaProps;
        private static ITranslators _translators;
        private static IViewPanelService _viewPanel;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// The getters do no checks and return null for any unset slot, for example Cache before
        /// CreateDefaultServices or after ClearServices.
        /// </summary>
        public static ICacheService Cache { get { return _cache; } }
        public static IDialogService Dialog { get { return _dialog; } }
        public static IDispatcher Dispatcher { get { return _dispatcher; } }
        public static ILogService Log { get { return _log; } }
        public static IGeneralService General { get { return _general; } }
        public static IProcessService Process { get { return _process; } }
        public static IPropertyService Property { get { return _property; } }
        public static IStatusService Status { get { return _status; } }
        public static ISolreliaProps SolreliaProps { get { return _solreliaProps; } }
        public static ITranslators Translators { get { return _translators; } }
        public static IViewPanelService ViewPanel { get { return _viewPanel; } }

        #endregion // Properties
    }
}
