namespace Zennetia.Navigation.Types
{
    /// <summary>
    /// Defines the types of place lists contained within a driver's settings.
    /// </summary>
    public enum PlacesListType
    {
        /// <summary>
        /// RecentPlaces is value 0, the default list.
        /// </summary>
        RecentPlaces,
        Favourites,
    }
}
