/*
 * Screen kinds passed to ITrafficManager.OnEnterView; None means no view.
 */
namespace Zennetia.Navigation.Mapping
{
    public enum ViewType
    {
        None,
        ArrivalView,
        FollowMeView,
        GuidanceView,
        LocationView,
        RecentPlacesView,
        FavouritesView,
        RouteOverView,
        SearchView,
    }
}
