namespace Zennetia.Navigation.RouteReporting
{
    /// <summary>
    /// One sample of a route's status for the route-status monitor's data source (the guidance
    /// that produces it fills it).
    /// </summary>
    public class RouteStatusMonitorData
    {
    }
}
