namespace Zennetia.Navigation.Guidance.Events
{
    /// <summary>Asks the place store for all the places it keeps.</summary>
    public class GetAllPersistedNavSitesEvent
    {
    }
}
