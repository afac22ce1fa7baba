/*
 * Route status monitor that exposes only whether it is enabled.
 */
namespace Zennetia.Navigation.RouteReporting
{
    public interface IRouteStatusMonitor
    {
        bool IsEnabled { get; }
    }
}
