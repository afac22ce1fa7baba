/*
 * Internal signature that produces a map resource monitor without arguments.
 */
namespace Zennetia.Navigation.Mapping
{
    internal delegate IMapResourceMonitor MapResourceMonitorFactory();
}
