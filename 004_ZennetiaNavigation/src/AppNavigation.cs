using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TinyIoC;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Traffic;
using Zennetia.Navigation.Abstractions;
using Zennetia.Navigation.Announcer;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Core.Gps;
using Zennetia.Navigation.CustomerLocationSearch;
using Zennetia.Navigation.CustomMarkerSearch;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Guidance.Persistence;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.LocationSearch;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Mapping;
using Zennetia.Navigation.Media;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.PoiSearch;
using Zennetia.Navigation.RouteReporting;
using Zennetia.Navigation.RouteReporting.NavMon;
using Zennetia.Navigation.Routing;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.SQLitePersistence.Migration;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation
{
    /// <summary>
    /// The app's navigation: where positions come from, the places kept, the navigation manager
    /// with its sessions (GeoBase routing over the installed map data, or GeoStream online), the
    /// searches, speed alerts, traffic and the map; the map page (the default page), the places
    /// pages and the settings page. The device's speech and sounds (INavAnnouncer, IAudio) are the
    /// platform's, registered before the app starts.
    /// </summary>
    public partial class App
    {
        LocationService _locationService;
        NavSitePersistence _navSites;
        NavigationManager _navigationManager;
        MotionManager _motionManager;
        LocationSearchViewModel _locationSearch;
        IMarkerSearchManager _markerSearchManager;
        MapResourceManager _mapResourceManager;
        MapboxMapResourceCache _mapResourceCache;
        TrafficManager _trafficManager;
        GeoStreamRepositoryProxy _geoStreamRepository;

        /// <summary>The navigation manager, for the page that shows the guidance and the route reports.</summary>
        public static INavigationManager NavigationManager => _app?._navigationManager;

        void RegisterNavigation()
        {
            var container = TinyIoCContainer.Current;
            var storage = _platform.ResourcePath();
            var databasePath = Path.Combine(storage, DatabaseMigrator.DatabaseFileName);
            // ILocationSource must already be registered; Resolve throws otherwise.
            var locationSource = container.Resolve<ILocationSource>();
            // Looked up at each call, so the platform's speech and sounds can be registered after
            // this; yields null when absent.
            INavAnnouncer Announcer() => container.TryResolve(out INavAnnouncer announcer) ? announcer : null;
            IAudio Audio() => container.TryResolve(out IAudio audio) ? audio : null;

            // The migration steps are registered before the persistence objects open the database.
            NavSitePersistence.RegisterMigration();
            MarkerCategoryPersistence.RegisterMigration();
            // The limit is read each time it is needed, so a changed preference applies.
            _navSites = new NavSitePersistence(databasePath, () => _preferences.Get<int>(Preferences.MaxNumRecentPlaces));
            container.Register<INavSitePersistence>(_navSites);

            // Positions: the GPS the location settings ask for; the device's is where the device says it is.
            var gpsFactory = new GpsFactory(() => new FixedLocationGps(() => locationSource.Location), () => storage);
            _locationService = new LocationService(gpsFactory, _preferences, _eventBus, _mainThreadInvoker, () => locationSource.Location);
            container.Register<IGpsFactory>(gpsFactory);
            container.Register<ILocationService>(_locationService);
            // GPS setup runs after registration, so anything resolving ILocationService gets the
            // configured service.
            _locationService.SetupGpsFromPreferences();
            // Every preference change is posted on the bus and passed to the location service.
            _preferences.OnPreferencesChangedEvent += (sender, args) =>
            {
                _eventBus.Post(new PreferenceChanged(args.Key));
                _locationService.OnPreferenceChanged(args.Key);
            };

            _motionManager = new MotionManager(_eventBus, _preferences, Announcer, Audio);
            container.Register<IMotionManager>(_motionManager);
            var reverseGeoCoder = new Guidance.ReverseGeoCoder();
            container.Register<IReverseGeoCoder>(reverseGeoCoder);
            var vehicleSpecSource = new VehicleSpecSource(_preferences);
            container.Register<IVehicleSpecSource>(vehicleSpecSource);

            // Online routing (GeoStream) while switched on and signed in; onboard over the map data installed.
            _geoStreamRepository = new GeoStreamRepositoryProxy(_preferences, _eventBus,
                new GeoStreamRepositoryFactory(_eventBus, new SynchronousTimeout()), new GeostreamTokenRefreshCooldown(), new WorkerThreadTimer(), this);
            container.Register<IGeoStreamRepository>(_geoStreamRepository);
            var traffic = new AggregateTrafficProvider(new LiveTrafficProvider(new HereApi.HereApi(_preferences), new LiveTrafficSourceFactory(), _locationService), null);
            var trafficFactory = new TrafficFactory();
            var strategyInfoFactory = new RoutingStrategyInfoFactory(_preferences);
            // A navigator is made for each session. The map data repository is looked up at that
            // time, so newly installed data is used; it is null when none is installed. GeoStream
            // is passed only when the proxy holds a GeoStreamRepository.
            Navigator CreateNavigator(IGps gps)
            {
                var navigator = new Navigator(gps, CultureInfo.CurrentCulture, _geoStreamRepository.Unwrap().MatchUnsafe(r => r as GeoStreamRepository, () => null),
                    MapDataRepository(), _translator, TimeSpan.FromSeconds(_preferences.RoutingRemoteTimeoutSeconds))
                {
                    MessagesBundle = GeoBase.Settings.MessagesBundle,
                };
                var info = strategyInfoFactory.CreateRouteStrategy(0, new RoutingSettingsService(_preferences).GetRoutingSettings());
                // Traffic is applied only if the routing settings want live or historic traffic
                // and GetTraffic yields some, taken at the navigator's creation time.
                if (info.UseLiveTraffic || info.UseHistoricTraffic)
                {
                    trafficFactory.GetTraffic(traffic, info, DateTime.UtcNow).IfSome(t => new TrafficRouting(t).setUpRouteStrategy(navigator.OnboardStrategy));
                }
                return navigator;
            }
            NavSessionFactory sessions = (id, vehicleStatus, silentMode) => new NavSession(id, vehicleStatus, silentMode, CreateNavigator, _eventBus,
                Announcer(), new StreetAnalyzer(container.Resolve<IReverseGeoCoder>(), location => DataQuery.QuerySpeedLimit(location, vehicleSpecSource.GetVehicleSpec())),
                new NotificationCoordinator(_preferences), _preferences);

            // The NavMon client is registered in StartBackOffice, which must run before this.
            var navMonClient = container.Resolve<NavMon.INavMonClient>();
            var timeService = new TimeService();
            // The data sources read _navigationManager through lambdas, because it is assigned
            // only below.
            var routeStatus = new RouteStatusMonitor(navMonClient,
                new EtaMonitor(new EtaMonitorDataSource(() => _navigationManager), timeService, _preferences, new WorkerThreadTimer(), _platform),
                new LocationMonitor(new LocationMonitorDataSource(() => _navigationManager), _preferences, new RoutePositionEncoder(), timeService,
                    new ReactiveConcurrencyProvider(), _platform),
                _preferences, timeService);
            _navigationManager = new Guidance.NavigationManager(sessions, () => _locationService.Gps, _eventBus, _preferences, () => _navSites,
                vehicleSpecSource, routeStatus, _motionManager);
            // Initialized before it is registered, so resolvers never get an uninitialized
            // manager.
            _navigationManager.Initialize();
            container.Register<INavigationManager>(_navigationManager);

            // Searches: the map data, NavMon (suggestions, POIs, markers), customer locations.
            var searcher = new LocationSearcher(new LocationSearchFactory(MapDataRepository));
            container.Register<ILocationSearcher>(searcher);
            _eventBus.Register(new MapDataSubSearchSource(_eventBus, searcher));
            _eventBus.Register(new NavMonSubSearchSource(_eventBus, () => _commsLayer.NavMon));
            _eventBus.Register(new PoiSearchManager(_eventBus, (suggestion, poiTypes) => suggestion.ToNavSite(poiTypes)));
            _markerSearchManager = new MarkerSearchManager(() => _commsLayer.NavMon, _eventBus, new MarkerCategoryPersistence(databasePath));
            container.Register(_markerSearchManager);
            // _commsLayer is passed as is and must already be set by StartBackOffice.
            var customLocations = new CustomLocationSearcher(_commsLayer, () => container.Resolve<Comms.IRestApiClient>());
            _locationSearch = new LocationSearchViewModel(searcher, customLocations, () => _commsLayer.NavMon, _markerSearchManager,
                _navigationManager, _eventBus, _preferences, _mainThreadInvoker, () => _locationService.Location);

            // The map: tiles and styles from the GeoStream tile server, the renderer's offline cache.
            var tileServer = new MapTileServer(_eventBus, _preferences);
            // The renderer's offline cache sits beside the map data in storage.
            _mapResourceCache = new MapboxMapResourceCache(() => Path.Combine(storage, "mbgl-offline.db"));
            container.Register<IMapResourceCache>(_mapResourceCache);
            _mapResourceManager = new MapResourceManager(_eventBus, _mainThreadInvoker, _preferences, _mapResourceCache, tileServer);
            container.Register<IMapResourceManager>(_mapResourceManager);
            _eventBus.Register(new DataTaskMonitor(_eventBus));
            _trafficManager = new TrafficManager(_eventBus);
            container.Register<ITrafficManager>(_trafficManager);

            PageBuilders[DefaultPageKey] = BuildMapPage;
            PageBuilders["/pages/frameheader/favorites"] = () => new PlacesPage(PlacesListType.Favourites, _navSites, _navigationManager);
            PageBuilders["phrase/recent_places"] = () => new PlacesPage(PlacesListType.RecentPlaces, _navSites, _navigationManager);
            PageBuilders["/pages/navbar/settings"] = () => new SettingsPage(_preferences, _dataManager, _nightModeDetector, _translator, _eventBus,
                _mapResourceCache, _platform, _mainThreadInvoker);
        }

        /// <summary>The installed map data, as one repository (none when no map data is installed); the queries' default.</summary>
        LocalRepository MapDataRepository()
        {
            // Existing folders are tried in the given order. The first with any entries wins and
            // becomes Repository.Default as well. A folder that fails to open is logged and
            // skipped.
            foreach (var folder in _dataManager.GetRootDataDirectories().Where(Directory.Exists))
            {
                try
                {
                    var repository = new MultiRepository(folder);
                    if (repository.Count > 0) return (LocalRepository)(Repository.Default = repository);
                }
                catch (Exception e)
                {
                    Logger.Log($"No map data in {folder}: {e.Message}");
                }
            }
            return null;
        }

        Page BuildMapPage()
        {
            var mapDelegate = new InteractiveMapDelegate { TrafficManager = _trafficManager };
            var guidance = new GuidanceViewModel(_mainThreadInvoker, new LoadTypeViewModel(), mapDelegate, action => _mainThreadInvoker.Run(action),
                new ImageSourceFactory(), new RouteDetailsViewModel(), _navigationManager, _eventBus,
                TinyIoCContainer.Current.TryResolve(out INavAnnouncer announcer) ? announcer : null, new ColorSchemeService(),
                new ReactiveConcurrencyProvider(), _preferences, new Lazy<IRouteFeedback>(() => new RouteFeedback(_commsLayer.NavMon)),
                () => new Feedback.FeedbackModelFactory(_preferences), _platform, _translator, _trafficManager, null);
            guidance.GPSUpdate += orientation => mapDelegate.SetVehicle(orientation.Location, orientation.Heading);
            // Without a route drawn, the camera follows the vehicle where the location service has it.
            void FollowGps(IGps gps)
            {
                // A null GPS gets no handler.
                if (gps != null) gps.Update += (sender, e) => _mainThreadInvoker.Run(() =>
                {
                    // Once a route path is drawn, this handler leaves the camera alone.
                    if (mapDelegate.RoutePath.Count == 0) mapDelegate.SetVehicle(_locationService.Location, _locationService.LastValidHeading);
                });
            }
            FollowGps(_locationService.Gps);
            // Each new GPS source gets its own follow handler.
            _locationService.GpsSourceChanged += FollowGps;
            var map = new MapboxMap(_mapResourceManager, mapDelegate, _mainThreadInvoker, new ColorSchemeService(), _eventBus, _preferences);
            // The map starts in the current mode and follows each palette change.
            map.IsNightMode = ColorPalette.CurrentMode == NightMode.Night;
            ColorPalette.PaletteChanged += palette => map.IsNightMode = ColorPalette.CurrentMode == NightMode.Night;
            var widgets = new MapWidgets(mapDelegate, _mainThreadInvoker, _eventBus, _translator);
            return new MapPage(_locationSearch, guidance, new MapViewModel(() => _navSites, _preferences), _navigationManager, _navSites,
                _preferences, _translator, map, widgets, _motionManager);
        }
    }
}
