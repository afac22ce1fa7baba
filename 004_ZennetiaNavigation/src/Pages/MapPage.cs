using System.Linq;
using LanguageExt;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Mapping;
using Zennetia.Navigation.PoiSearch;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.Pages
{
    /// <summary>
    /// The app's main page: the destination search (and its results) above the map, and while a
    /// route is driven the guidance: the route message, the next steps, the time and distance to
    /// go, the road the vehicle is on, the speed alert, hours of service; the driver can stop, keep
    /// the destination as a favourite, say how the route was (once, on arrival: a bad route opens
    /// the reasons) and close the arrival. A destination from before a restart is offered to resume.
    /// </summary>
    public class MapPage : ContentPage
    {
        readonly LocationSearchViewModel _search;
        readonly GuidanceViewModel _guidance;
        readonly MapViewModel _map;
        readonly INavigationManager _navigationManager;
        readonly INavSitePersistence _places;
        readonly IPreferenceService _preferences;
        readonly ITranslator _translator;
        readonly StackLayout _results = new StackLayout();
        readonly StackLayout _guidancePanel;
        readonly Label _searchError = new Label { AutomationId = "MapPage.SearchError" };
        readonly Button _resume;
        readonly Button _favourite;
        readonly Button _done;
        readonly Button _goodRoute;
        readonly Button _badRoute;
        readonly ContentView _routeFeedback = new ContentView();

        public MapPage(LocationSearchViewModel search, GuidanceViewModel guidance, MapViewModel map, INavigationManager navigationManager,
            INavSitePersistence places, IPreferenceService preferences, ITranslator translator, View mapView, MapWidgets mapWidgets,
            MotionManager motionManager)
        {
            _search = search;
            _guidance = guidance;
            _map = map;
            _navigationManager = navigationManager;
            _places = places;
            _preferences = preferences;
            _translator = translator;
            this.BindText(App.DefaultPageKey);

            // Only the search action is wired; the row's other three actions do nothing here.
            var searchRow = new SearchRow(() => { }, () => { }, () => { }, search.Search) { BindingContext = search };
            // The placeholder is set as a text key and translated once, here.
            searchRow.Search.Placeholder = translator.Translate(searchRow.Search.Placeholder);
            var searchButton = Button("phrase/search", "MapPage.Search", search.Search);
            // The lock may change off the main thread. A locked vehicle disables both the search
            // row and the search button.
            motionManager.MotionLockChanged += locked => Device.BeginInvokeOnMainThread(() => searchRow.IsEnabled = searchButton.IsEnabled = !locked);
            _searchError.SetBinding(Label.TextProperty, nameof(LocationSearchViewModel.ErrorMessage));
            _searchError.BindingContext = search;
            search.ResultsChanged += ShowResults;
            mapWidgets.SearchPOIs += search.SearchPois;
            mapWidgets.SearchCustomMarkers += search.SearchMarkers;
            mapWidgets.RemovePOIs += search.Clear;
            mapWidgets.RemoveCustomMarkers += search.Clear;

            var message = new MessagePanel(guidance, "CurrentPalette.DarkText");
            var directions = new DirectionsView(guidance, navigationManager);
            // These views get their layout and appearing calls once, here, when the page is built.
            directions.UpdateLayout();
            var duration = new DurationView(guidance, new Helpers.DistanceFormatter(true), new TimeSpanFormatter(), "CurrentPalette.DarkText",
                "Guidance.DistanceRemaining", "Guidance.TimeRemaining");
            duration.ConfigHorizontalLayout(BadgeButton.DefaultSize);
            var road = new CurrentRoadBoxView(guidance);
            road.OnAppearing();
            var stop = Button("phrase/stop_navigation", "MapPage.Stop", () => navigationManager.QueueStop());
            _favourite = Button("phrase/add_favourite", "MapPage.Favourite", MakeDestinationFavourite);
            _done = Button("phrase/finish_arrival", "MapPage.Done", navigationManager.FinalizeArrival);
            // A good route sends its feedback at once. CloseRouteFeedback then hides both route
            // buttons.
            _goodRoute = Button("feedback/route/good", "MapPage.GoodRoute", () => guidance.CreatePositiveRouteFeedbackViewModel(CloseRouteFeedback).SendFeedbackCommand.Execute(null));
            _badRoute = Button("feedback/route/bad", "MapPage.BadRoute", () =>
            {
                // Setting this content opens the reasons, and UpdateGuidance then hides the good
                // and bad buttons.
                _routeFeedback.Content = new NegativeFeedbackView(guidance.CreateNegativeRouteFeedbackViewModel(CloseRouteFeedback), editor => { });
                UpdateGuidance();
            });
            _guidancePanel = new StackLayout { IsVisible = false, Children = { message, directions, duration, road, _routeFeedback,
                new StackLayout { Orientation = StackOrientation.Horizontal, Children = { stop, _favourite, _goodRoute, _badRoute, _done } } } };
            // Only changes to the state, the route or arrival refresh the panel.
            guidance.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(GuidanceViewModel.State) || e.PropertyName == GuidanceViewModel.RoutePropertyName
                    || e.PropertyName == nameof(GuidanceViewModel.IsAtDestination)) UpdateGuidance();
            };
            // The state may change off the main thread.
            navigationManager.StateChanged += state => Device.BeginInvokeOnMainThread(UpdateGuidance);

            _resume = Button("phrase/resume_navigation", "MapPage.Resume", Resume);
            // Resume is offered only if the app was navigating before the restart and a
            // destination was kept.
            _resume.IsVisible = map.WasNavigating && map.Destination.IsSome;

            // The overlay must exist before the map layer grid takes it as a child.
            mapWidgets.MapOverlay = new AbsoluteLayout();
            var mapLayer = new Grid { Children = { mapView, mapWidgets, mapWidgets.MapOverlay } };
            mapWidgets.SetMapControlStatusFactory(() => new MapControlStatus
            {
                ShouldEnablePoiSearch = true,
                IsSearchingPois = search.SearchMethod == SearchMethod.SearchByPoiType,
                ShouldEnableCustomMarkerSearch = true,
                IsSearchingMarkers = search.SearchMethod == SearchMethod.SearchAllMarkerCategories,
            });
            // The control box joins the overlay the first time it is shown. The Contains check
            // keeps it from being added twice.
            mapWidgets.OnMapControlBoxStatusChanged += shown => { if (shown && !mapWidgets.MapOverlay.Children.Contains(mapWidgets.MapControlBox)) mapWidgets.MapOverlay.Children.Add(mapWidgets.MapControlBox); };
            var top = new StackLayout
            {
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { new ContentView { Content = searchRow, HorizontalOptions = LayoutOptions.FillAndExpand }, searchButton } },
                    _searchError, _results, _resume, _guidancePanel, new SpeedAlertView(),
                },
            };
            // The hours-of-service view is added only here, when the page is built.
            if (App.ShouldShowHos && App.HosView != null) top.Children.Add(App.HosView);
            Content = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Star } },
                Children = { { top, 0, 0 }, { mapLayer, 0, 1 } },
            };
            // Sets the panel and button visibility before the page first shows.
            UpdateGuidance();
        }

        static Button Button(string key, string automationId, System.Action action)
        {
            var button = new Button { AutomationId = automationId, Command = new Command(action) };
            button.BindText(key);
            return button;
        }

        void ShowResults()
        {
            _results.Children.Clear();
            var results = _search.Results.ToList();
            if (results.Count == 0) return;
            var list = new PoiListView(results, _search.VehicleLocation, _preferences, _translator);
            list.OnPoiSelected += _search.Select;
            list.OnClose += _search.Clear;
            _results.Children.Add(list);
        }

        void UpdateGuidance()
        {
            // Any state other than Stopped counts as navigating, even when IsNavigating is false.
            var navigating = _navigationManager.IsNavigating || _navigationManager.State != NavigatorStateAutomata.State.Stopped;
            _guidancePanel.IsVisible = navigating;
            // Once navigation starts, the resume button stays hidden; nothing shows it again.
            if (navigating) _resume.IsVisible = false;
            // Without a destination, or with one already a favourite, the button is hidden.
            _favourite.IsVisible = _navigationManager.Destination.Match(d => !d.IsFavourite, () => false);
            _done.IsVisible = _navigationManager.State == NavigatorStateAutomata.State.Arrived;
            // Leaving the arrival resets the flag, so the next arrival asks about the route again.
            if (!_done.IsVisible) _guidance.IsFeedbackSentFromGuidanceView = false;
            // The route question shows only on arrival, and only until it is answered or the
            // reasons are open.
            _goodRoute.IsVisible = _badRoute.IsVisible = _done.IsVisible && !_guidance.IsFeedbackSentFromGuidanceView && _routeFeedback.Content == null;
        }

        /// <summary>The driver's word on the route is given (or the reasons cancelled): it is not asked again for this arrival.</summary>
        void CloseRouteFeedback()
        {
            _guidance.IsFeedbackSentFromGuidanceView = true;
            _routeFeedback.Content = null;
            UpdateGuidance();
        }

        /// <summary>The destination driven to is kept among the favourites.</summary>
        void MakeDestinationFavourite()
        {
            _navigationManager.Destination.IfSome(destination =>
            {
                // Only a NavSite can be saved; other destinations are left as they are.
                if (!(destination is NavSite site)) return;
                site.IsFavourite = true;
                _places.Save(site);
            });
            // Refreshes the panel so the favourite button hides once the destination is a
            // favourite.
            UpdateGuidance();
        }

        /// <summary>Navigation goes on to the destination of before the restart.</summary>
        void Resume()
        {
            // The button hides before the destination is queued.
            _resume.IsVisible = false;
            _map.Destination.IfSome(destination => _navigationManager.QueueSetDestination(Optional<INavSite>(destination), None));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This is set on every appearance of the page.
            _guidance.IsInGuidanceView = true;
        }
    }
}
