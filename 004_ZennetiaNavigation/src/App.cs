using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TinyIoC;
using Zennetia.Navigation.AppRequests;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.NightDetection;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.SQLitePersistence.Migration;
using Zennetia.Navigation.SQLitePersistence.Migration.DataAccess;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.UI.Helpers;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.ViewModels.Migration;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation
{
    /// <summary>
    /// The navigation app. It registers the services, migrates the database, then shows the login
    /// page, or the main page (the menu drawer over a navigation page) when a login is stored.
    /// Menu keys open the pages registered in PageBuilders; a key without a page opens a
    /// placeholder that names it.
    /// </summary>
    public partial class App : Application, IMainPage
    {
        public const string DefaultPageKey = "/pages/navbar/map";
        public const string MapDataPageKey = "phrase/map_region";

        static App _app;

        readonly IPlatform _platform;
        readonly IInvoker _mainThreadInvoker;
        readonly IPreferenceService _preferences;
        readonly ITranslator _translator;
        readonly IEventBus _eventBus;
        readonly IIntent _intent;
        readonly INightModeDetector _nightModeDetector;
        FlyoutPage _shell;
        NavigationPage _navigation;
        ContentPage _menuPage;
        string _currentKey;

        /// <summary>
        /// The page behind each menu key. A page that joins the build adds its line in RegisterPages.
        /// </summary>
        public static readonly Dictionary<string, Func<Page>> PageBuilders = new Dictionary<string, Func<Page>>();

        public App(IPlatform platform, IInvoker mainThreadInvoker, ILocationSource locationSource, IIntent intent)
        {
            _app = this;
            _platform = platform;
            _mainThreadInvoker = mainThreadInvoker;
            _intent = intent;

            Logger.LogFilePath = Path.Combine(platform.ResourcePath(), "navigation.log");
            Preferences.Initialize(platform.ResourcePath());
            Util.Util.SetIPlatform(platform);
            _translator = new Translator(Path.Combine(platform.AuxillaryDataPath, Translator.TableFileName));
            // Defaults read their overlay from the platform's data path.
            Zennetia.Navigation.Platform.Initialize(platform, _translator);
            Defaults.Initialize(platform);
            // The style map is static and filled by each construction; a second App (a restart
            // within the process) starts it afresh.
            StyleHelper.__uiElementTypeMap.Clear();
            StyleHelper.ConstructResourceDictionary(Resources);

            var container = TinyIoCContainer.Current;
            _eventBus = new EventBus();
            _preferences = new MainPreferenceService();
            container.Register(platform);
            container.Register(mainThreadInvoker);
            container.Register(locationSource);
            container.Register(intent);
            container.Register(_translator);
            container.Register(_eventBus);
            container.Register(_preferences);
            _translator.Locale = _preferences.LocaleType;

            // The palette follows the night-mode rule: fixed day or night, or auto by daylight.
            _nightModeDetector = new NightModeDetector(locationSource, new DaytimeCalculator(), new WorkerThreadTimer());
            _nightModeDetector.OnModeChanged += mode => _mainThreadInvoker.Run(() => ColorPalette.SetMode(mode));
            container.Register(_nightModeDetector);
            _preferences.OnPreferencesChangedEvent += (sender, args) =>
            {
                if (args.Key == Preferences.NightMode) _nightModeDetector.SetMode(_preferences.NightMode);
            };
            _nightModeDetector.SetMode(_preferences.NightMode);

            RegisterPages();
            StartBackOffice();
            RegisterNavigation();

            var databasePath = Path.Combine(platform.ResourcePath(), DatabaseMigrator.DatabaseFileName);
            var migration = Task.Run(() => new DatabaseMigrator(() => new SQLiteLowLevelDatabase(databasePath)).Migrate());
            MainPage = new MigrationPage(new MigrationPageViewModel(this, mainThreadInvoker, migration, new DeleteDatabaseWorkflow(databasePath)));
        }

        /// <summary>Puts the MainMenu drawer (Views/MainMenu.cs, see AppMainMenu.cs) on the menu page.</summary>
        partial void BuildMenu(MainMenuViewModel viewModel);

        partial void MarkActiveMenuEntry(string title);

        void RegisterPages()
        {
            RegisterAppData();
        }

        public static IColorScheme CurrentPalette => ColorPalette.CurrentPalette;

        /// <summary>Hours of service are shown when a HOS source is there: the device's HOS service, or a simulation switched on.</summary>
        public static bool ShouldShowHos => _app != null && (_app._hosListener != null || _app._preferences.IsDummyHosEnabled || _app._preferences.IsDummyBelbemexHosEnabled);

        /// <summary>The Usabilla feedback SDK is not part of this build.</summary>
        public static bool IsUsabillaSupported() => false;

        /// <summary>A driver is signed in while the stored login token has not expired.</summary>
        public bool IsLoggedIn
        {
            get
            {
                if (string.IsNullOrEmpty(_preferences.LoginToken)) return false;
                var expiry = Preferences.Get<string>(Preferences.TokenExpiry);
                return !DateTime.TryParse(expiry, null, System.Globalization.DateTimeStyles.RoundtripKind, out var expiresAt)
                       || expiresAt > DateTime.UtcNow;
            }
        }

        /// <summary>After the migration: the main page when signed in, else the login page.</summary>
        public void GoToDefaultPage()
        {
            ResumeBackOffice();
            if (IsLoggedIn) EnterApp();
            else ShowLogin();
        }

        void ShowLogin()
        {
            _shell = null;
            _navigation = null;
            MainPage = new LoginPage(new LoginViewModel(_preferences, _mainThreadInvoker, _platform, _eventBus));
        }

        public static void EnterApp()
        {
            var app = _app;
            var viewModel = new MainMenuViewModel(app._preferences, app._intent);
            viewModel.Init();
            app._menuPage = new ContentPage { Title = app._translator.Translate("/pages/navbar/menu"), BindingContext = viewModel };
            app.BuildMenu(viewModel);
            app._navigation = new NavigationPage(app.BuildPage(DefaultPageKey));
            app._currentKey = DefaultPageKey;
            app._shell = new FlyoutPage
            {
                Flyout = app._menuPage,
                Detail = app._navigation,
            };
            app.MainPage = app._shell;
        }

        public static void Logout()
        {
            _app._preferences.ResetDriverDetails();
            _app.ShowLogin();
        }

        Page BuildPage(string key)
        {
            if (PageBuilders.TryGetValue(key, out var build)) return build();
            var title = _translator.Translate(key);
            return new ContentPage
            {
                Title = title,
                Content = new StackLayout
                {
                    Padding = new Thickness(24),
                    Children =
                    {
                        new Label { Text = title, FontAttributes = FontAttributes.Bold },
                        new Label { Text = _translator.Translate("phrase/page_not_in_build") },
                    }
                }
            };
        }

        /// <summary>Opens the page of a menu key as the new root of the main page.</summary>
        public static void SetPage(string key)
        {
            _app._currentKey = key;
            SetRoot(_app.BuildPage(key));
            _app.MarkActiveMenuEntry(_app._translator.Translate(key));
        }

        public static void SetPage(Page page)
        {
            _app._currentKey = null;
            SetRoot(page);
        }

        static void SetRoot(Page page)
        {
            if (_app._shell == null) EnterApp();
            _app._navigation = new NavigationPage(page);
            _app._shell.Detail = _app._navigation;
            HideDrawer();
        }

        public static void PushPage(Page page)
        {
            if (_app._navigation != null) _app._navigation.PushAsync(page);
            else _app.MainPage.Navigation.PushModalAsync(page);
        }

        /// <summary>A page's own back arrow goes back as the phone's back key does.</summary>
        public static void PopPage() => NavigateBack();

        /// <summary>
        /// Back: the previous page of the stack, or from another menu page the default page.
        /// </summary>
        public static void NavigateBack()
        {
            if (_app._navigation != null && _app._navigation.Navigation.NavigationStack.Count > 1) _app._navigation.PopAsync();
            else if (_app.MainPage.Navigation.ModalStack.Count > 0) _app.MainPage.Navigation.PopModalAsync();
            else if (_app._shell != null && _app._currentKey != DefaultPageKey) SetPage(DefaultPageKey);
        }

        public static void HideDrawer()
        {
            if (_app._shell != null) _app._shell.IsPresented = false;
        }

        public static void GoToPlaces(PlacesListType placesListType)
        {
            SetPage(placesListType == PlacesListType.Favourites ? "/pages/frameheader/favorites" : "phrase/recent_places");
        }

        public static Page BuildMapDataListPage() => _app.BuildPage(MapDataPageKey);
    }
}
