namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// This delegate is used to give notification of changes in a NavigationManager's state.
    /// </summary>
    public delegate void NotificationDelegate(object sender, NavigationEvent desc);
}
