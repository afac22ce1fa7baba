using System.Linq;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Types;
using Xamarin.Forms;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.Pages
{
    /// <summary>
    /// The favourites, or the recent places (newest first): a place opens the route to it (on the
    /// map page); a recent place can be made a favourite; a place can be removed from the list.
    /// </summary>
    public class PlacesPage : ContentPage
    {
        readonly PlacesListType _type;
        readonly INavSitePersistence _places;
        readonly INavigationManager _navigationManager;
        readonly StackLayout _list = new StackLayout();
        readonly Label _empty = new Label();

        public PlacesPage(PlacesListType type, INavSitePersistence places, INavigationManager navigationManager)
        {
            _type = type;
            _places = places;
            _navigationManager = navigationManager;
            this.BindText(type == PlacesListType.Favourites ? "/pages/frameheader/favorites" : "phrase/recent_places");
            _empty.BindText(type == PlacesListType.Favourites ? "places/no_favourites" : "places/no_recent_places");
            Content = new ScrollView { Content = new StackLayout { Padding = new Thickness(UISizeManager.ScaledX(10)), Children = { _empty, _list } } };
            // Built once here and rebuilt by Fill after each change made on this page.
            Fill();
        }

        void Fill()
        {
            // Cleared first, so each rebuild replaces the rows rather than adding to them.
            _list.Children.Clear();
            // The store's date order is kept; only the filter decides which list a place is on.
            var places = _places.LoadAllByDate()
                .Where(place => _type == PlacesListType.Favourites ? place.IsFavourite : place.IsRecentPlace)
                .ToList();
            _empty.IsVisible = places.Count == 0;
            foreach (var place in places)
            {
                var name = new Label { Text = place.FirstLine, FontAttributes = FontAttributes.Bold };
                var details = new Label { Text = place.AddressDetails };
                var row = new StackLayout { Children = { name, details } };
                var go = place;
                row.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Go(go)) });
                var buttons = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Only recent places that are not favourites yet get the add button; the
                // favourites list offers removal alone.
                if (_type == PlacesListType.RecentPlaces && !place.IsFavourite)
                {
                    // The place Id in each automation id keeps the buttons of different rows
                    // apart.
                    buttons.Children.Add(Button("phrase/add_favourite", $"Places.Favourite.{place.Id}", () =>
                    {
                        go.IsFavourite = true;
                        _places.Save(go);
                        // Rebuilt so the add button is gone now that the place is a favourite.
                        Fill();
                    }));
                }
                buttons.Children.Add(Button("phrase/remove", $"Places.Remove.{place.Id}", () => Remove(go)));
                _list.Children.Add(new StackLayout { Children = { row, buttons } });
            }
        }

        static Button Button(string key, string automationId, System.Action action)
        {
            var button = new Button { AutomationId = automationId, Command = new Command(action) };
            button.BindText(key);
            return button;
        }

        /// <summary>
        /// Off this list: a favourite stays a recent place (and the reverse); a place on neither
        /// list goes from the store.
        /// </summary>
        void Remove(NavSite place)
        {
            if (_type == PlacesListType.Favourites) place.IsFavourite = false;
            else place.IsRecentPlace = false;
            // A place still on the other list is saved with the change; one on neither is deleted.
            if (place.IsFavourite || place.IsRecentPlace) _places.Save(place);
            else _places.Delete((int)place.Id);
            Fill();
        }

        void Go(NavSite place)
        {
            // The default page is set first; the destination is then queued for the navigation
            // manager.
            App.SetPage(App.DefaultPageKey);
            _navigationManager.QueueSetDestination(Optional<INavSite>(place), None);
        }
    }
}
